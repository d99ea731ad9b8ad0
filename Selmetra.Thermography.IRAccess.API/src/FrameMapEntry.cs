namespace Selmetra.Thermography.IRAccess
{
	public interface FrameMapEntry
	{
		int  GetMSReading();
		int  GetFrameIndex();
		/// <summary>
		/// Shifts the timestamp by the given adjustment.
		/// </summary>
		void AdjustTimestamp(int adjustment);

		/// <summary>
		/// Kinds of frame a frame-map entry stands for, as the entry's frame-type byte holds them.
		/// </summary>
		enum FRAME_TYPE
		{
			FRAME_TYPE_IMAGE = 0,
			FRAME_TYPE_INTERNALTEST_UNTIMESTAMPED = 1
		}
	}
}
