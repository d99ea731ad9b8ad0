using System.Text;
namespace Selmetra.Thermography.IRAccess
{
	/// <summary>
	/// Represents a single, ordered entry in the frame mapping XML.
	/// </summary>
	public class FrameMapEntry_Implementation : FrameMapEntry
	{
		private int _msReading;
		private int _frameIndex;
		private long _blockPositionInMKVFile;
		private byte _frameType;



		/// <summary>
		/// The getters return the values exactly as set; only AdjustTimestamp changes one after
		/// construction.
		/// </summary>
		public int GetMSReading()
		{
			return _msReading;
		}
		public int GetFrameIndex()
		{
			return _frameIndex;
		}
		public long GetBlockPositionInMKVFile()
		{
			return _blockPositionInMKVFile;
		}
		public byte GetFrameType()
		{
			return _frameType;
		}

		public FrameMapEntry_Implementation(int msReading, int frameIndex, long blockPositionInMKVFile, byte frameType)
		{
			_msReading = msReading;
			_frameIndex = frameIndex;
			_blockPositionInMKVFile = blockPositionInMKVFile;
			_frameType = frameType;
		}

		/// <summary>
		/// Renders as "(frameIndex,msReading)", e.g. "(12,480)", so the file position and frame
		/// type never appear in the text.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();

			sb.Append("(" + _frameIndex.ToString() + "," + _msReading.ToString() + ")");

			return sb.ToString();
		}

		/// <summary>
		/// Adjust the timestamp by a small value to overcome a limitation of the MKV file format.
		/// </summary>
		public void AdjustTimestamp(int msReadingAdjustment)
		{
			// The adjustment is added, so a negative value moves the timestamp earlier; no range
			// check is made.
			_msReading += msReadingAdjustment;
		}


	}
}
